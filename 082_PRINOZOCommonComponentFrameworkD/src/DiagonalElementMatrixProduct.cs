using PRINOZO.Common.Extensions.System;
using MathNet.Numerics.LinearAlgebra;

namespace PRINOZO.Common.ComponentFramework.Data {
    /// <summary>
    /// Compute the matrix product of two matrices where computing the full matrix product is pointless.  Because only the diagonalized
    /// resultant is used by the caller, this just computes the diagonal elements.
    /// </summary>
    public class DiagonalElementMatrixProduct : IDiagonalProduct {
        /// <summary>
        /// Singleton instance, lazily initialized. Don't make me read-only.
        /// </summary>
        private static DiagonalElementMatrixProduct _common;
        /// <summary>
        /// Singleton instance, created on first use.
        /// </summary>
        public static IDiagonalProduct Common { get => ThreadSafe.LazyInit(ref _common, () => new DiagonalElementMatrixProduct()); }

        /// <summary>
        /// Public so that callers can create their own instance besides Common.
        /// </summary>
        public DiagonalElementMatrixProduct() {}

        /// <summary>
        /// Compute the diagonal elements of the matrix product of two matrices, A*B, assuming that matrix A and B have
        /// non-overlapping and compatible indices.
        /// </summary>
        /// <param name="matrixA">Matrix A represented as a sparse matrix</param>
        /// <param name="matrixB">Matrix B represented as a sparse matrix</param>
        public Matrix<System.Numerics.Complex> MultiplyDiagonal(Matrix<System.Numerics.Complex> matrixA, Matrix<System.Numerics.Complex> matrixB) {
            // The inner length is the shorter of the shared dimensions, so mismatched inputs are
            // truncated and never throw.
            int size = System.Math.Min(matrixA.ColumnCount, matrixB.RowCount);
            // For a 3x4 A and a 4x2 B, this gives a 2x2 result with two diagonal entries.
            int indexCount = System.Math.Min(matrixA.RowCount, matrixB.ColumnCount);
            System.Numerics.Complex[] newDiagonal = new System.Numerics.Complex[indexCount];
            for (var ix = 0; ix < indexCount; ix++) {
                System.Numerics.Complex sum = 0;
                for (int jx = 0; jx < size; jx++) {
                    // Only element (ix, ix) of A*B is formed, at O(n*m) cost instead of the full
                    // product.
                    sum += matrixA[ix, jx] * matrixB[jx, ix];
                }

                newDiagonal[ix] = sum;
            }

            // The sparse identity is overwritten by SetDiagonal, and the off-diagonal entries stay
            // zero.
            Matrix<System.Numerics.Complex> result = Matrix<System.Numerics.Complex>.Build.SparseIdentity(indexCount);
            result.SetDiagonal(newDiagonal);
            return result;
        }
    }
}
