using MathNet.Numerics.LinearAlgebra;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Computes only the diagonal of a matrix product.
    /// </summary>
    public interface IDiagonalProduct
    {
        Matrix<System.Numerics.Complex> MultiplyDiagonal(Matrix<System.Numerics.Complex> matrixA, Matrix<System.Numerics.Complex> matrixB);
    }
}
