using System;
using System.Numerics;

namespace CYNORIA.FenleRel
{
    /// <summary>
    /// Represents a matrix over the complex numbers and provides basic math operations on them
    /// </summary>
    public sealed class ComplexMatrix : Matrix<Complex>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexMatrix"/> class.
        /// </summary>
        /// <param name="height">The height of the matrix.</param>
        /// <param name="width">The width of the matrix.</param>
        public ComplexMatrix(Int32 height, Int32 width) : base(Allocate(height, width))
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexMatrix"/> class.
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        private ComplexMatrix(Complex[][] matrix) : base(matrix)
        {

        }


        /// <summary>
        /// Performs the dot product of the given matrix and vector.
        /// </summary>
        /// <param name="matrix">The left-hand-side matrix.</param>
        /// <param name="vector">The right-hand-side vector.</param>
        /// <returns>The vector holding the dot product of each row with the given vector.</returns>
        /// <exception cref="ArgumentNullException">matrix</exception>
        /// <exception cref="ArgumentNullException">vector</exception>
        /// <exception cref="ArgumentOutOfRangeException">vector</exception>
        public static ComplexVector DotProduct(ComplexMatrix matrix, ComplexVector vector)
        {
            // Each result element is the unconjugated sum of row[i] * vector[i]. The vector length
            // must equal the column count.
            if (matrix == null)
                throw new ArgumentNullException(nameof(matrix));

            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            if (matrix.ColumnCount != vector.Length)
                throw new ArgumentOutOfRangeException(nameof(vector));

            var result = new ComplexVector(matrix.RowCount);

            // Every row is copied into a new vector by the indexer before the product is taken.
            for (var i = 0; i < matrix.RowCount; i++)
                result[i] = ComplexVector.DotProduct(matrix[i], vector);

            return result;
        }


        /// <summary>
        /// Gets or sets the row vector at the specified index.
        /// </summary>
        public new ComplexVector this[Int32 index]
        {
            get
            {
                if (index < 0 || index > RowCount)
                    throw new ArgumentOutOfRangeException(nameof(index));

                // The getter returns a copy, so writing to the returned vector does not change the
                // matrix.
                var vector = new ComplexVector(ColumnCount);

                for (var i = 0; i < ColumnCount; i++)
                    vector[i] = this[index, i];

                return vector;
            }

            set
            {
                if (index < 0 || index > RowCount)
                    throw new ArgumentOutOfRangeException(nameof(index));

                if ((object)value == null)
                    throw new ArgumentNullException(nameof(value));

                if (value.Length != ColumnCount)
                    throw new ArgumentException("value has an invalid length.");

                // The setter copies the values element by element into the row, so the matrix
                // keeps no reference to the passed vector.
                for (var i = 0; i < ColumnCount; i++)
                    this[index, i] = value[i];
            }
        }
        /// <summary>
        /// Returns a new matrix with every imaginary part negated. This matrix is not changed.
        /// </summary>
        public ComplexMatrix ConjugateMatrix {
            get {
                var matrix = new ComplexMatrix(RowCount, ColumnCount);

                for (var row = 0; row < RowCount; row++)
                {
                    for (var column = 0; column < ColumnCount; column++)
                    {
                        matrix[row, column] = new Complex(this[row, column].Real, -1 * this[row, column].Imaginary);
                    }
                }

                return matrix;
            }
        }

        /// <summary>
        /// Returns a new ColumnCount-by-RowCount matrix in which element (r, c) becomes (c, r).
        /// This matrix is not changed.
        /// </summary>
        public ComplexMatrix TransposedMatrix
        {
            get
            {
                var transMatrix = new ComplexMatrix(ColumnCount, RowCount);

                for (var row = 0; row < RowCount; row++)
                {
                    for (var column = 0; column < ColumnCount; column++)
                    {
                        transMatrix[column, row] = this[row, column];
                    }
                }

                return transMatrix;
            }
        }


        /// <summary>
        /// Calculates the maximum difference in magnitude of elements of two Complex Matrix objects.
        /// </summary>
        /// <param name="lhs">The lhs Complex Matrix object.</param>
        /// <param name="rhs">The RHS Complex Matrix Object.</param>
        /// <returns>A tuple containing the max magnitude of difference and its location in indecies. 
        /// If both matrices are same, function returns a Tuple(0,-1,-1).
        /// The first -1 represents the row index and the next -1 represents the column index.
        /// <exception cref="ArgumentNullException"><paramref name="lhs"/>, <paramref name="rhs"/></exception>
        /// <exception cref="ArgumentException"><paramref name="lhs"/>and <paramref name="rhs"/> needs to have the same dimensions.</exception>
        /// </returns>
        public static Tuple<Complex, int, int> MaxDifference(ComplexMatrix lhs, ComplexMatrix rhs)
        {
            if (lhs == null)
                throw new ArgumentNullException(nameof(lhs));

            if (rhs == null)
                throw new ArgumentNullException(nameof(rhs));

            if (lhs.RowCount != rhs.RowCount || lhs.ColumnCount != rhs.ColumnCount)
                throw new ArgumentException("The dimensions of both matrices must be the same.");


            // The indices stay -1 and the magnitude stays 0 when no element differs by more than
            // zero, including for empty matrices.
            var maxRowIndex = -1;
            var maxColumnIndex = -1;
            double max = 0;
            for (var row = 0; row < lhs.RowCount; row++)
            {
                for (var column = 0; column < lhs.ColumnCount; column++)
                {
                    var diff = Complex.Abs(lhs[row, column] - rhs[row, column]);
                    // The strict comparison keeps the first location in row-major order when
                    // several differences tie.
                    if (diff > max)
                    {
                        max = diff;
                        maxRowIndex = row;
                        maxColumnIndex = column;
                    }
                }
            }
            // The magnitude is a real number returned as a Complex with a zero imaginary part.
            return new Tuple<Complex, int, int>((Complex)max,maxRowIndex, maxColumnIndex);
        }

        /// <summary>
        /// Converts the given matrix to a ComplexMatrix instance
        /// </summary>
        /// <param name="matrix">The matrix to convert</param>
        public static implicit operator ComplexMatrix(Complex[][] matrix)
        {
            return new ComplexMatrix(matrix);
        }

        /// <summary>
        /// Converts the given real matrix to a ComplexMatrix instance
        /// </summary>
        /// <param name="matrix">The matrix to convert</param>
        public static explicit operator ComplexMatrix(DoubleMatrix matrix)
        {

            // Each real entry becomes a Complex value with a zero imaginary part.
            var complexmatrix = new ComplexMatrix(matrix.RowCount,matrix.ColumnCount);
            for (var row = 0; row < matrix.RowCount; row++)
            {
                for (var column = 0; column < matrix.ColumnCount; column++)
                {
                    complexmatrix[row, column] = new Complex(matrix[row, column],0);
                }
            }
            return complexmatrix;
        }
        /// <summary>
        /// Defines the AND '&amp;' operation of two Complex matrices element-wise.
        /// </summary>
        /// <param name="matrix1">The first Complex Matrix Object</param>
        /// <param name="matrix2">The second Complex Matrix Object to and with.</param>
        /// <returns>The result of ANDing two complex matrices element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArithmeticException">
        ///     Cannot and two matrices of different dimension. AND two complex matrices element-wise
        /// </exception>
        public static ComplexMatrix operator &(ComplexMatrix matrix1, ComplexMatrix matrix2)
        {
            if (matrix1 == null)
                throw new ArgumentNullException(nameof(matrix1));

            if (matrix2 == null)
                throw new ArgumentNullException(nameof(matrix2));

            if (matrix1.RowCount != matrix2.RowCount || matrix1.ColumnCount != matrix2.ColumnCount)
                throw new ArithmeticException("Cannot add two vectors of different length.");
            var matrix3 = new ComplexMatrix(matrix1.RowCount,matrix1.ColumnCount);

            for (var row = 0; row < matrix1.RowCount; row++)
            {
                for (var column = 0; column < matrix1.ColumnCount; column++)
                {
                    // Only the real parts take part. Each is truncated toward zero to an int, the
                    // imaginary parts are discarded, and the int result becomes a real Complex.
                    // Example: 5.9 & 3.2 becomes 5 & 3, which is 1.
                    matrix3[row, column] = (int)matrix1[row, column].Real & (int)matrix2[row, column].Real;
                }
            }

            return matrix3;
        }
        /// <summary>
        /// Defines the AND &amp; operation of a Complex matrix with a double value element-wise.
        /// </summary>
        /// <param name="matrix1">The Complex Matrix Object</param>
        /// <param name="value">The double value to AND with.</param>
        /// <returns>The result of ANDing a complex matrix with a value element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexMatrix operator &(ComplexMatrix matrix1, double value)
        {
            // The double is truncated toward zero to an int before the AND. Example: 6.7 becomes
            // 6.
            return matrix1 & (int) value;
        }
        /// <summary>
        /// Defines the AND '&amp;' operation of a Complex matrix with a 32-bit integer value element-wise.
        /// </summary>
        /// <param name="matrix1">The Complex Matrix Object</param>
        /// <param name="value">The 32-bit integer value to AND with.</param>
        /// <returns>The result of ANDing a complex matrix with a 32-bit integer element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexMatrix operator &(ComplexMatrix matrix1, int value)
        {
            if (matrix1 == null)
                throw new ArgumentNullException(nameof(matrix1));
            var matrix2 = new ComplexMatrix(matrix1.RowCount, matrix1.ColumnCount);

            for (var row = 0; row < matrix1.RowCount; row++)
            {
                for (var column = 0; column < matrix1.ColumnCount; column++)
                {
                    // The real part is truncated to an int and ANDed with the value. The imaginary
                    // part of the result is zero.
                    matrix2[row, column] = (int)matrix1[row, column].Real & value;
                }
            }

            return matrix2;
        }

        /// <summary>
        /// Defines the Add(+) operation of a complex value with a Complex matrix element-wise.
        /// </summary>
        /// <param name="matrix">The Complex matrix Object</param>
        /// <param name="value">The Complex value to add with.</param>
        /// <returns>The result of adding a complex value with a ComplexMatrix element-wise.</returns>
        public static ComplexMatrix operator +(ComplexMatrix matrix, Complex value)
        {
            // All element-wise operators write into a freshly allocated array and wrap it, so
            // neither operand is changed.
            var result = Allocate(matrix.RowCount, matrix.ColumnCount);

            for (var row = 0; row < matrix.RowCount; row++)
            {
                for (var column = 0; column < matrix.ColumnCount; column++)
                {
                    result[row][column] = matrix[row, column] + value;
                }
            }

            return new ComplexMatrix(result);
        }
        /// <summary>
        /// Defines the Add(+) operation of a complex value with a Complex matrix element-wise.
        /// </summary>
        /// <param name="value">The complex value to add with.</param>
        /// <param name="matrix">The Complex matrix to add to.</param>
        /// <returns>The result of adding a Complex value with a Complex matrix element-wise.</returns>
        public static ComplexMatrix operator +(Complex value, ComplexMatrix matrix)
        {
            return matrix + value;
        }
        /// <summary>
        /// Defines the Add(+) operation of two Complex matrices element-wise.
        /// </summary>
        /// <param name="matrix1">The first Complex matrix Object</param>
        /// <param name="matrix2">The second Complex matrix Object to add to.</param>
        /// <returns>The result of adding two Complex matrices element-wise.</returns>
        /// <exception cref="InvalidOperationException">Cannot add two matrices of different dimension.</exception>
        public static ComplexMatrix operator +(ComplexMatrix matrix1, ComplexMatrix matrix2)
        {
            // Row and column counts must both match, otherwise an exception is thrown before any
            // allocation.
            if (matrix1.ColumnCount != matrix2.ColumnCount || matrix1.RowCount != matrix2.RowCount)
                throw new InvalidOperationException("Both matrices must have the same dimensions.");

            var result = Allocate(matrix1.RowCount, matrix1.ColumnCount);

            for (var row = 0; row < matrix1.RowCount; row++)
            {
                for (var column = 0; column < matrix1.ColumnCount; column++)
                {
                    result[row][column] = matrix1[row, column] + matrix2[row, column];
                }
            }

            return new ComplexMatrix(result);
        }
        /// <summary>
        /// Defines the Subtract(-) operation of the Complex matrix with a Complex value element-wise.
        /// </summary>
        /// <param name="matrix">The Complex matrix Object</param>
        /// <param name="value">The complex value to subtract with.</param>
        /// <returns>The result of subtracting a complex value with a Complex matrix element-wise.</returns>
        public static ComplexMatrix operator -(ComplexMatrix matrix, Complex value)
        {
            var result = Allocate(matrix.RowCount, matrix.ColumnCount);

            for (var row = 0; row < matrix.RowCount; row++)
            {
                for (var column = 0; column < matrix.ColumnCount; column++)
                {
                    result[row][column] = matrix[row, column] - value;
                }
            }

            return new ComplexMatrix(result);
        }
        /// <summary>
        /// Defines the Subtraction(-) operation of a complex value with a Complex matrix element-wise.
        /// </summary>
        /// <param name="value">The Complex value</param>
        /// <param name="matrix">The Complex matrix.</param>
        /// <returns>The result of subtracting a Complex matrix from a Complex value element-wise.</returns>
        public static ComplexMatrix operator -(Complex value, ComplexMatrix matrix)
        {
            var result = Allocate(matrix.RowCount, matrix.ColumnCount);

            for (var row = 0; row < matrix.RowCount; row++)
            {
                for (var column = 0; column < matrix.ColumnCount; column++)
                {
                    result[row][column] = value - matrix[row, column];
                }
            }

            return new ComplexMatrix(result);
        }
        /// <summary>
        /// Defines the Subtraction(-) operation of two Complex matrices element-wise.
        /// </summary>
        /// <param name="matrix1">The first Complex matrix Object</param>
        /// <param name="matrix2">The second Complex matrix Object to subtract.</param>
        /// <returns>The result of subtracting two Complex matrices element-wise.</returns>
        /// <exception cref="InvalidOperationException">Cannot subtract two matrices of different dimension.</exception>
        public static ComplexMatrix operator -(ComplexMatrix matrix1, ComplexMatrix matrix2)
        {
            if (matrix1.ColumnCount != matrix2.ColumnCount || matrix1.RowCount != matrix2.RowCount)
                throw new InvalidOperationException("Both matrices must have the same dimensions.");

            var result = Allocate(matrix1.RowCount, matrix1.ColumnCount);

            for (var row = 0; row < matrix1.RowCount; row++)
            {
                for (var column = 0; column < matrix1.ColumnCount; column++)
                {
                    result[row][column] = matrix1[row, column] - matrix2[row, column];
                }
            }

            return new ComplexMatrix(result);
        }

        /// <summary>
        /// Defines the Multiplication(*) operation of a Complex value and Complex matrix element-wise.
        /// </summary>
        /// <param name="matrix">The Complex matrix Object</param>
        /// <param name="value">The Complex value to multiply with.</param>
        /// <returns>The result of multiplying a Complex value and Complex matrix element-wise.</returns>
        public static ComplexMatrix operator *(ComplexMatrix matrix, Complex value)
        {
            var result = Allocate(matrix.RowCount, matrix.ColumnCount);

            for (var row = 0; row < matrix.RowCount; row++)
            {
                for (var column = 0; column < matrix.ColumnCount; column++)
                {
                    result[row][column] = matrix[row, column] * value;
                }
            }

            return new ComplexMatrix(result);
        }

    /// <summary>
    /// Defines the Multiplication(*) operation of a Complex value and Complex matrix element-wise.
    /// </summary>
    /// <param name="value">The Complex value</param>
    /// <param name="matrix">The Complex matrix to multiply to.</param>
    /// <returns>The result of multiplying a Complex value andoComplex matrix element-wise.</returns>
    public static ComplexMatrix operator *(Complex value, ComplexMatrix matrix)
    {
        return matrix * value;
    }
    /// <summary>
    /// Defines the Multiplication(*) operation of a double value and Complex matrix element-wise.
    /// </summary>
    /// <param name="value">The double value</param>
    /// <param name="matrix">The Complex matrix to multiply to.</param>
    /// <returns>The result of multiplying a double value and a Complex matrix element-wise.</returns>
    public static ComplexMatrix operator *(double value, ComplexMatrix matrix)
    {
        var result = Allocate(matrix.RowCount, matrix.ColumnCount);

        for (var row = 0; row < matrix.RowCount; row++)
        {
            for (var column = 0; column < matrix.ColumnCount; column++)
            {
                // The double is promoted to a Complex with a zero imaginary part.
                result[row][column] = matrix[row, column] * value;
            }
        }

        return new ComplexMatrix(result);
    }
    /// <summary>
    /// Defines the Multiplication(*) operation of a Complex matrix and double value element-wise.
    /// </summary>
    /// <param name="matrix">The Complex matrix Object</param>
    /// <param name="value">The double value to multiply with.</param>
    /// <returns>The result of multiplying a Complex matrix and double value element-wise.</returns>
    public static ComplexMatrix operator *(ComplexMatrix matrix, double value)
    {
        var result = Allocate(matrix.RowCount, matrix.ColumnCount);

        for (var row = 0; row < matrix.RowCount; row++)
        {
            for (var column = 0; column < matrix.ColumnCount; column++)
            {
                result[row][column] = value * matrix[row, column];
            }
        }

        return new ComplexMatrix(result);
    }
    /// <summary>
    /// Defines the Multiplication(*) operation of a Complex vector and Complex matrix element-wise.
    /// </summary>
    /// <param name="matrix">The Complex matrix Object</param>
    /// <param name="vector">The Complex vector to multiply with.</param>
    /// <returns>The result of multiplying a Complex vector and Complex matrix element-wise.</returns>
    /// <exception cref="ArgumentNullException">matrix</exception>
    /// <exception cref="ArgumentNullException">vector</exception>
    /// <exception cref="ArgumentOutOfRangeException">matrix</exception>
    public static ComplexMatrix operator *(ComplexVector vector, ComplexMatrix matrix)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            if (matrix == null)
                throw new ArgumentNullException(nameof(matrix));

            // The vector length must equal the column count, because it is multiplied element-wise
            // with each row.
            if (vector.Length != matrix.ColumnCount)
                throw new ArgumentOutOfRangeException(nameof(matrix));

            var result = new ComplexMatrix(matrix.RowCount, matrix.ColumnCount);

            for (var row = 0; row < matrix.RowCount; row++)
            {
                // Each row is multiplied element-wise with the vector, so the result keeps the
                // matrix's shape. No matrix-vector product is formed.
                result[row] = vector * matrix[row];
            }

            return result;
        }
        /// <summary>
        /// Defines the Multiplication(*) operation of a Complex vector and Complex matrix element-wise.
        /// </summary>
        /// <param name="matrix">The Complex matrix Object</param>
        /// <param name="vector">The Complex vector to multiply with.</param>
        /// <returns>The result of multiplying a Complex vector and Complex matrix element-wise.</returns>
        /// <exception cref="ArgumentNullException">matrix</exception>
        /// <exception cref="ArgumentNullException">vector</exception>
        /// <exception cref="ArgumentOutOfRangeException">matrix</exception>
        public static ComplexMatrix operator *(ComplexMatrix matrix, ComplexVector vector)
        {
            // Element-wise multiplication commutes, so this just reuses the vector-first overload.
            return vector * matrix;
        }


        /// <summary>
        /// Defines the Division(/) operation of the Complex matrix with a Complex value element-wise.
        /// </summary>
        /// <param name="matrix">The Complex matrix Object</param>
        /// <param name="value">The Complex value to divide with.</param>
        /// <returns>The result of dividing a Complex matrix with a complex value element-wise.</returns>
        public static ComplexMatrix operator /(ComplexMatrix matrix, Complex value)
        {
            var result = Allocate(matrix.RowCount, matrix.ColumnCount);

            for (var row = 0; row < matrix.RowCount; row++)
            {
                for (var column = 0; column < matrix.ColumnCount; column++)
                {
                    // Division by a zero Complex follows System.Numerics rules and throws no
                    // exception.
                    result[row][column] = matrix[row, column] / value;
                }
            }

            return new ComplexMatrix(result);
        }
        /// <summary>
        /// Defines the Division(/) operation of a complex value with a Complex matrix element-wise.
        /// </summary>
        /// <param name="value">The Complex value</param>
        /// <param name="matrix">The Complex matrix.</param>
        /// <returns>The result of dividing a Complex value with a Complex matrix element-wise.</returns>
        public static ComplexMatrix operator /(Complex value, ComplexMatrix matrix)
        {
            var result = Allocate(matrix.RowCount, matrix.ColumnCount);

            for (var row = 0; row < matrix.RowCount; row++)
            {
                for (var column = 0; column < matrix.ColumnCount; column++)
                {
                    result[row][column] = value / matrix[row, column];
                }
            }

            return new ComplexMatrix(result);
        }

        /// <summary>
        /// This is a deep copy of the element values into a new jagged array.
        /// </summary>
        public override Matrix<Complex> Clone()
        {
            var clone = Allocate(RowCount, ColumnCount);

            for (var row = 0; row < RowCount; row++)
            {
                for (var column = 0; column < ColumnCount; column++)
                {
                    clone[row][column] = this[row, column];
                }
            }

            return (ComplexMatrix)clone;
        }
    }
}
