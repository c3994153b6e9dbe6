using System.Numerics;

namespace CYNORIA.FenleRel
{
    /// <summary>
    /// Wrapper class around the Complex type
    /// </summary>
    public sealed class ComplexScalar : Scalar<Complex>
    {
        /// <summary>
        /// Instances come only from the implicit conversion from Complex.
        /// </summary>
        private ComplexScalar(Complex value) : base(value)
        {

        }

        /// <summary>
        /// Creates and returns a new instance that is a clone of this instance
        /// </summary>
        /// <returns>A clone of this instance</returns>
        public override Scalar<Complex> Clone()
        {
            // Complex is a value type, so the clone holds an independent copy of the value.
            return new ComplexScalar(Value);
        }

        /// <summary>
        /// Implicitly cast a <see cref="Complex"/> to a <see cref="ComplexScalar"/>.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        public static implicit operator ComplexScalar(Complex value)
        {
            // The conversion into the wrapper is implicit, while the conversion back out is
            // explicit.
            return new ComplexScalar(value);
        }

        /// <summary>
        /// Explicitly cast a <see cref="ComplexScalar"/> to a <see cref="Complex"/>.
        /// </summary>
        /// <param name="scalar">The scalar to cast.</param>
        public static explicit operator Complex(ComplexScalar scalar)
        {
            // Unwraps the stored value.
            return scalar.Value;
        }
    }
}
